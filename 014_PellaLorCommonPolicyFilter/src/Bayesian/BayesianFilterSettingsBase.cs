/*
 * Base settings for Bayesian filters, holding one probability threshold. The binary form writes
 * its own BASE_VERSION ahead of the value and reads that embedded number back, ignoring the
 * version argument. JSON uses a single FilterThreshold attribute. Subclasses supply the reported
 * version, the default threshold, cloning and validation; they can extend the cache key by
 * overriding AddProcessingResultCacheKeyMemberVariables.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.Bayesian
{
    [Serializable]
    public abstract class BayesianFilterSettingsBase : PellaLor.Common.Data.Settings, IMailFilterSettings
    {
        //-------------------------------------------------------------------------
        private const uint BASE_VERSION = 1;

        private double _filterThreshold;

        protected BayesianFilterSettingsBase()
        {
            // Calls the abstract DefaultFilterThreshold from the base constructor, so an override
            // runs before the subclass constructor body and must not rely on fields that body
            // sets.
            _filterThreshold = DefaultFilterThreshold;
        }

        protected BayesianFilterSettingsBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // The version argument is overwritten by the number embedded in the data, so the base
            // block is read independently of the subclass's Version; any value other than 1 leaves
            // the threshold unchanged.
            version = reader.ReadUInt32(BASE_VERSION);
            if (version == BASE_VERSION)
            {
                _filterThreshold = reader.ReadDouble(DefaultFilterThreshold);
            }
        }

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // Written before the threshold so DeserializeObjectDataCallback reads it first.
            writer.Write(BASE_VERSION);
            writer.Write(_filterThreshold);
        }

        public override uint Version
        {
            // Reports the subclass's version, while the base block carries its own BASE_VERSION
            // inside the data.
            get { return InternalVersion; }
        }

        public void JsonSerialize( JsonWriter writer )
        {
            writer.Serialize(
                writer.CreateAttributeSerializer( "FilterThreshold", _filterThreshold, true ) );
        }

        public void JsonDeserialize( JsonReader reader )
        {
            reader.Deserialize(
                reader.CreateAttributeDeserializer( "FilterThreshold", v => _filterThreshold = v, DefaultFilterThreshold, true ) );
        }

        internal double FilterThreshold
        {
            get { return _filterThreshold; }
            set { _filterThreshold = value; }
        }

        /// <summary>
        /// Virtual so subclasses can add their own fields to the result cache key.
        /// </summary>
        public virtual void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            cacheKeyBuilder.Append(_filterThreshold);
        }

        protected abstract uint InternalVersion { get; }
        protected abstract double DefaultFilterThreshold { get; }
        public abstract IMailFilterSettings Clone();
        public abstract bool Validate();
    }
}
