/*
 * Lets the configuration data set pass through .NET serialization as a single byte array, written
 * by GetObjectData and read back by the private constructor.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Data.Schemas
{
    [Serializable]
    public sealed class DistributedServerConfigurationEx : DistributedServerConfiguration, ISerializable
    {
        public DistributedServerConfigurationEx()
        {
        }

        DistributedServerConfigurationEx(SerializationInfo info, StreamingContext context)
        {
            // The "_" key must match the key that GetObjectData writes.
            AdoNetHelper.DeserializeTypedDataSet(this, (byte[])info.GetValue("_", typeof(byte[])));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_", AdoNetHelper.SerializeTypedDataSet(this));
        }
    }
}
