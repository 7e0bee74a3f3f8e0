/*
 * Makes the typed notification data set binary-serializable by storing the whole data set as one
 * byte array under the key "_". GetObjectData writes that array, and the private constructor
 * rebuilds the instance from it.
 */
namespace PellaLor.SMTP.Data.Schemas
{
    using System;
    using PellaLor.Common.Data.Schemas;
    using PellaLor.Common.IO.Serialization;
    using PellaLor.Common.Plugin.v1.Notifications;

    using System.Runtime.Serialization;

    [Serializable]
    public sealed class NotificationListEx : NotificationList, ISerializable
    {
        public NotificationListEx()
            : base()
        { 
        }

        private NotificationListEx(SerializationInfo info, StreamingContext context) 
        {
            AdoNetHelper.DeserializeTypedDataSet(this, (Byte[])info.GetValue("_", typeof(Byte[])));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(
                "_",
                AdoNetHelper.SerializeTypedDataSet(this));
        }
    }
}
