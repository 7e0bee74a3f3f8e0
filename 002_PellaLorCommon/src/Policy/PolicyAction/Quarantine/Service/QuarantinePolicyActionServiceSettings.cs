using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Service
{
    /// <summary>
    /// Settings of the quarantine service. The service keeps no settings of its own (retention,
    /// notification hours and rights are those of the quarantine actions of each policy), so the
    /// object only tells the servers of the grid that the service's settings were (re)loaded.
    /// </summary>
    [Serializable]
    public sealed class QuarantinePolicyActionServiceSettings : FastSerializableObject, IPluginServiceSettings
    {
        private const uint VERSION = 1;

        public QuarantinePolicyActionServiceSettings()
        {
        }

        private QuarantinePolicyActionServiceSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void SerializeObjectData(SerializationWriter writer)
        {
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
        }

        public uint Version
        {
            get { return VERSION; }
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize();
        }

        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize();
        }

        public IPluginServiceSettings Clone()
        {
            return new QuarantinePolicyActionServiceSettings();
        }

        public bool Validate()
        {
            return true;
        }
    }
}
