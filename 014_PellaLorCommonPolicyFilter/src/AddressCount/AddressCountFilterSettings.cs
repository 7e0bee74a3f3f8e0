/*
 * Holds the address count filter's settings: the To threshold, the Cc threshold and the flag to
 * expand distribution groups. They travel in a binary version-1 layout written and read in the
 * fixed order To, Cc, flag. They also travel as three named JSON attributes. The same three values
 * feed the result-cache key. Clone copies them, and Validate bounds both thresholds to 0 through
 * 1000 inclusive. Setters do not check ranges; Validate is the only range check.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.AddressCount
{
    [Serializable]
    public sealed class AddressCountFilterSettings : PellaLor.Common.Data.Settings, IMailFilterSettings
    {
        //-------------------------------------------------------------------------
        private const uint VERSION = 1;
        /// <summary>
        /// Defaults are 10 addresses for each field with expansion off; they also serve as the
        /// fallbacks when binary or JSON data lacks a value.
        /// </summary>
        private const int DEFAULT_MAIL_TO_COUNT_THRESHOLD = 10;
        private const int DEFAULT_CC_COUNT_THRESHOLD = 10;
        private const bool DEFAULT_EXPAND_DISTRIBUTION_GROUPS = false;

        /// <summary>
        /// Inclusive bounds used by Validate for both thresholds.
        /// </summary>
        internal const int MAX_COUNT = 1000;
        internal const int MIN_COUNT = 0;

        /// <summary>
        /// Starts false through the C# default for bool, matching
        /// DEFAULT_EXPAND_DISTRIBUTION_GROUPS.
        /// </summary>
        private bool _expandDistributionGroups;
        private int _mailToThresholdCount = DEFAULT_MAIL_TO_COUNT_THRESHOLD;
        private int _ccThresholdCount = DEFAULT_CC_COUNT_THRESHOLD;

        //-------------------------------------------------------------------------
        public AddressCountFilterSettings() {}

        //-------------------------------------------------------------------------
        private AddressCountFilterSettings(AddressCountFilterSettings clone)
        {
            // Copies all three fields; any new field must be added here or clones lose it.
            _mailToThresholdCount = clone._mailToThresholdCount;
            _ccThresholdCount = clone._ccThresholdCount;
            _expandDistributionGroups = clone._expandDistributionGroups;
        }

        //-------------------------------------------------------------------------
        private AddressCountFilterSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        //-------------------------------------------------------------------------
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // Only version 1 is read; for any other version the fields keep their current values.
            if (version == 1)
            {
                // Read order must match SerializeObjectDataCallback's write order exactly.
                _mailToThresholdCount = reader.ReadInt32(DEFAULT_MAIL_TO_COUNT_THRESHOLD);
                _ccThresholdCount = reader.ReadInt32(DEFAULT_CC_COUNT_THRESHOLD);
                _expandDistributionGroups = reader.ReadBoolean(DEFAULT_EXPAND_DISTRIBUTION_GROUPS);
            }
        }

        //-------------------------------------------------------------------------
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // Write order To, Cc, flag defines the version 1 layout; changing it would misread
            // data already stored in that layout.
            writer.Write(_mailToThresholdCount);
            writer.Write(_ccThresholdCount);
            writer.Write(_expandDistributionGroups);
        }

        //-------------------------------------------------------------------------
        public override uint Version
        {
            get { return VERSION; }
        }

        //-------------------------------------------------------------------------
        public void JsonSerialize( JsonWriter writer )
        {
            // Attribute names, spelled as they stand, must match those in JsonDeserialize
            // character for character; renaming one would leave stored JSON unread and fall back
            // to defaults.
            writer.Serialize(
                writer.CreateAttributeSerializer( "MailToThresholdCound", _mailToThresholdCount, true ),
                writer.CreateAttributeSerializer( "CcThresholdCount", _ccThresholdCount, true ),
                writer.CreateAttributeSerializer( "ExpandDistributionGroups", _expandDistributionGroups, true )
                );
        }

        //-------------------------------------------------------------------------
        public void JsonDeserialize( JsonReader reader )
        {
            // Each attribute has a default argument, used as the fallback value for that field.
            reader.Deserialize(
                reader.CreateAttributeDeserializer( "MailToThresholdCound", v => _mailToThresholdCount = v, DEFAULT_MAIL_TO_COUNT_THRESHOLD, true ),
                reader.CreateAttributeDeserializer( "CcThresholdCount", v => _ccThresholdCount = v, DEFAULT_CC_COUNT_THRESHOLD, true ),
                reader.CreateAttributeDeserializer( "ExpandDistributionGroups", v => _expandDistributionGroups = v, DEFAULT_EXPAND_DISTRIBUTION_GROUPS, true )
                );
        }

        //-------------------------------------------------------------------------
        public int MailToThresholdCount
        {
            get { return _mailToThresholdCount; }
            set { _mailToThresholdCount = value; }
        }

        //-------------------------------------------------------------------------
        public int CcThresholdCound
        {
            // No range check here; a value outside 0 to 1000 is only caught by Validate.
            get { return _ccThresholdCount; }
            set { _ccThresholdCount = value; }
        }

        //-------------------------------------------------------------------------
        public bool ExpandDistributionGroups
        {
            get { return _expandDistributionGroups; }
            set { _expandDistributionGroups = value; }
        }

        //-------------------------------------------------------------------------
        public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            // All three values go into the key, so a cached filter result only matches when
            // thresholds and the expansion flag are identical.
            cacheKeyBuilder.Append(_mailToThresholdCount);
            cacheKeyBuilder.Append(_ccThresholdCount);
            cacheKeyBuilder.Append(_expandDistributionGroups);
        }

        //-------------------------------------------------------------------------
        public IMailFilterSettings Clone()
        {
            // Uses the private copy constructor, so the clone shares no state with this instance.
            return new AddressCountFilterSettings(this);
        }

        //---------------------------------
        public bool Validate()
        {
            // Example: To 1000 and Cc 0 are valid; To 1001 or Cc -1 fails. The expansion flag is
            // not checked.
            return (MIN_COUNT <= _mailToThresholdCount && _mailToThresholdCount <= MAX_COUNT)
                   && (MIN_COUNT <= _ccThresholdCount && _ccThresholdCount <= MAX_COUNT);
        }
    }
}
