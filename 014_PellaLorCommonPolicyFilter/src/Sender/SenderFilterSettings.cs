/*
 * Holds the sender filter's configuration: global e-mail and domain white- and blacklists, the
 * LockDown flag, the outbound-recipient whitelisting options and the number of trust days. These
 * fields pass through several paths that must be kept in step whenever a field is added: the copy
 * constructor behind Clone, JsonSerialize and JsonDeserialize, the processing-result cache key,
 * and Validate. Binary serialization is left to the Settings base class, and Version overrides its
 * format number.
 */
using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Parser.Spart.Scanners;
using PellaLor.Common.Parser;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Data;

namespace PellaLor.Common.Policy.Filter.Sender
{
    [Serializable]
    public sealed class SenderFilterSettings : PellaLor.Common.Data.Settings, IMailFilterSettings, IMailFilterProcessingResultCacheKeyBuilderParticipant, IJSONSerializableObject, ICloneable<IMailFilterSettings>, IAutomateSerialization
    {
        #region Fields 
        /// <summary>
        /// These defaults serve both as the field initializers and as the values passed to
        /// JsonDeserialize, so changing one here shifts both.
        /// </summary>
        private const int DEFAULT_TRUSTSENDER_DAYS = 10;
        private const bool DEFAULT_ALLOWWHITELISTOUTBOUNDEMAILADDRESSESOPTION = false;
        internal const bool DEFAULT_WHITELISTOUTBOUNDEMAILADDRESSES = true;

        internal bool LockDown = false;
        /// <summary>
        /// The four lists start as empty arrays rather than null, because ValidateList rejects a
        /// null list. An empty list is valid.
        /// </summary>
        internal string[] GlobalWhiteListEmails = new string[0];
        internal string[] GlobalWhiteListDomains = new string[0];
        internal string[] GlobalBlackListEmails = new string[0];
        internal string[] GlobalBlackListDomains = new string[0];
        internal bool AllowWhitelistOutboundEmailAddressesOption = DEFAULT_ALLOWWHITELISTOUTBOUNDEMAILADDRESSESOPTION;
        internal bool WhitelistOutboundEmailAddresses = DEFAULT_WHITELISTOUTBOUNDEMAILADDRESSES;
        /// <summary>
        /// Validate requires this to be zero or more; zero itself passes.
        /// </summary>
        internal int TrustSenderDays = DEFAULT_TRUSTSENDER_DAYS;

        /// <summary>
        /// This is the current binary format number returned by Version;
        /// DeserializeObjectDataCallback receives a version number alongside the reader.
        /// </summary>
        private const uint VERSION = 1;

        #endregion

        #region ctor
        public SenderFilterSettings()
            : base()
        {
        }

        /// <summary>
        /// Backs Clone. Scalars are assigned directly and each list is passed through
        /// CloneableHelper.Clone. The base is built with its parameterless constructor, so no
        /// base-class state is carried over here.
        /// </summary>
        private SenderFilterSettings(SenderFilterSettings clone)
            : base()
        {
            this.LockDown = clone.LockDown;
            this.GlobalWhiteListEmails = CloneableHelper.Clone(clone.GlobalWhiteListEmails);
            this.GlobalWhiteListDomains = CloneableHelper.Clone(clone.GlobalWhiteListDomains);
            this.GlobalBlackListEmails = CloneableHelper.Clone(clone.GlobalBlackListEmails);
            this.GlobalBlackListDomains = CloneableHelper.Clone(clone.GlobalBlackListDomains);
            this.WhitelistOutboundEmailAddresses = clone.WhitelistOutboundEmailAddresses;
            this.AllowWhitelistOutboundEmailAddressesOption = clone.AllowWhitelistOutboundEmailAddressesOption;
            this.TrustSenderDays = clone.TrustSenderDays;
        }

        /// <summary>
        /// Runtime serialization constructor; any reading is done by the base Settings constructor.
        /// </summary>
        private SenderFilterSettings(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region ISerializable
        /// <summary>
        /// Version 0 data returns right after the base has read it, and later versions also go only
        /// to the base, so no field of this class is read in this method.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (version == 0)
            {
                base.DeserializeObjectDataCallback(reader, version);
                return;
            }

            base.DeserializeObjectDataCallback(reader, version);
        }

        public override uint Version
        {
            get
            {
                return VERSION;
            }
        }
        #endregion

        #region IJSONSerializableObject
        public void JsonSerialize(JsonWriter writer)
        {
            // Attribute names differ from the field names: GlobalWhiteListEmails is written as
            // 'WhitelistEmails', and the Allow option uses the singular 'Address'. JsonDeserialize
            // must use exactly the same strings.
            writer.Serialize(
                new JsonAttributeSerializer[]
                {
                    writer.CreateAttributeSerializer("LockDown", this.LockDown, true),
                    writer.CreateAttributeSerializer("WhitelistEmails", this.GlobalWhiteListEmails, true),
                    writer.CreateAttributeSerializer("WhitelistDomains", this.GlobalWhiteListDomains, true),
                    writer.CreateAttributeSerializer("BlacklistEmails", this.GlobalBlackListEmails, true),
                    writer.CreateAttributeSerializer("BlacklistDomains", this.GlobalBlackListDomains, true),
                    writer.CreateAttributeSerializer("WhitelistOutboundEmailAddresses", this.WhitelistOutboundEmailAddresses, true),
                    writer.CreateAttributeSerializer("AllowWhitelistOutboundEmailAddressOption", this.AllowWhitelistOutboundEmailAddressesOption, true),
                    writer.CreateAttributeSerializer("TrustSenderDays", this.TrustSenderDays, true),
                }
            );
        }

        public void JsonDeserialize(JsonReader reader)
        {
            // Each deserializer pairs an attribute name with a setter delegate and a value equal
            // to that field's initial default (false, four empty arrays, true, false, 10). Lists
            // assigned here are not checked on the spot; Validate catches null arrays and empty
            // entries.
            reader.Deserialize(new JsonAttributeDeserializer[]
                {
                    reader.CreateAttributeDeserializer(
                        "LockDown",
                        delegate(bool v) { this.LockDown = v; },
                        false,
                        true
                    ),
                    reader.CreateAttributeDeserializer(
                        "WhitelistEmails",
                        delegate(string [] v) { this.GlobalWhiteListEmails = v; },
                        new string[0],
                        true
                    ),
                    reader.CreateAttributeDeserializer(
                        "WhitelistDomains",
                        delegate(string[] v) { this.GlobalWhiteListDomains = v; },
                        new string[0],
                        true
                    ),
                    reader.CreateAttributeDeserializer(
                        "BlacklistEmails",
                        delegate(string[] v) { this.GlobalBlackListEmails = v; },
                        new string[0],
                        true
                    ),
                    reader.CreateAttributeDeserializer(
                        "BlacklistDomains",
                        delegate(string[] v) { this.GlobalBlackListDomains = v; },
                        new string[0],
                        true
                    ),
                    reader.CreateAttributeDeserializer(
                        "WhitelistOutboundEmailAddresses",
                        delegate(bool v) { this.WhitelistOutboundEmailAddresses = v; },
                        DEFAULT_WHITELISTOUTBOUNDEMAILADDRESSES,
                        true
                    ),
                    reader.CreateAttributeDeserializer(
                        "AllowWhitelistOutboundEmailAddressOption",
                        delegate(bool v) { this.AllowWhitelistOutboundEmailAddressesOption = v; },
                        DEFAULT_ALLOWWHITELISTOUTBOUNDEMAILADDRESSESOPTION,
                        true
                    ),
                    reader.CreateAttributeDeserializer(
                        "TrustSenderDays",
                        delegate(int v) { this.TrustSenderDays = v; },
                        DEFAULT_TRUSTSENDER_DAYS,
                        true
                    ),
                }
            );
        }
        #endregion

        #region IMailFilterProcessingResultCacheKeyBuilderParticipant
        /// <summary>
        /// All eight fields are appended, so cached processing results are keyed on every setting.
        /// A new field that affects filtering must be appended here too, and the order of the
        /// appends is part of the key.
        /// </summary>
        public void AddProcessingResultCacheKeyMemberVariables(
            MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            cacheKeyBuilder.Append(this.GlobalWhiteListEmails);
            cacheKeyBuilder.Append(this.GlobalWhiteListDomains);
            cacheKeyBuilder.Append(this.GlobalBlackListEmails);
            cacheKeyBuilder.Append(this.GlobalBlackListDomains);
            cacheKeyBuilder.Append(this.WhitelistOutboundEmailAddresses);
            cacheKeyBuilder.Append(this.AllowWhitelistOutboundEmailAddressesOption);
            cacheKeyBuilder.Append(this.TrustSenderDays);
            cacheKeyBuilder.Append(this.LockDown);
        }
        #endregion

        #region ICloneable Members
        public IMailFilterSettings Clone()
        {
            return new SenderFilterSettings(this);
        }
        #endregion

        /// <summary>
        /// True only when all four lists pass ValidateList and TrustSenderDays is 0 or more; the
        /// boolean fields are not checked. Evaluation short-circuits, starting with the blacklist
        /// domains. Example: valid lists with TrustSenderDays = -1 give false.
        /// </summary>
        public bool Validate()
        {
            return ValidateList(GlobalBlackListDomains) &&
                ValidateList(GlobalBlackListEmails) &&
                ValidateList(GlobalWhiteListDomains) &&
                ValidateList(GlobalWhiteListEmails) &&
                TrustSenderDays >= 0;
        }

        /// <summary>
        /// A null list gives false, an empty array gives true, and any null or empty entry gives
        /// false. Whitespace-only entries such as " " pass. Example: {"x", ""} fails at the second
        /// entry.
        /// </summary>
        internal static bool ValidateList(string[] list)
        {
            if (list == null)
            {
                return false;
            }

            foreach (string e in list)
            {
                if (string.IsNullOrEmpty(e))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
