using PellaLor.Common.IO.Serialization.JSON;

using System;

namespace PellaLor.Enterprise.Administration.WebMethods.SystemNotifications.JSON
{
    /// <summary>
    /// One notice as sent to the browser. A timeout of 0 means it stays until dismissed.
    /// </summary>
    public sealed class SystemNotificationInfo : IJSONWritableObject, IJSONWritableObjectWithSurrogate, IComparable<SystemNotificationInfo>
    {
        #region fields
        private readonly EnterpriseMessageTypeEnum _messageType;
        private readonly string _message;
        private readonly int _timeout;
        private readonly NotificationTypeEnum _notificationType;
        #endregion fields

        #region constructor
        public SystemNotificationInfo(EnterpriseMessageTypeEnum messageType, NotificationTypeEnum notificationType, string message, int timeout = DEFAULT_TIMEOUT_MILLISECONDS)
        {
            _messageType = messageType;            
            _notificationType = notificationType;
            _message = message;
            _timeout = timeout;
        }
        #endregion constructor
        
        #region defaults        
        private const int DEFAULT_TIMEOUT = DEFAULT_TIMEOUT_MILLISECONDS;

        /// <summary>
        /// Shown for 30 seconds.
        /// </summary>
        public const int DEFAULT_TIMEOUT_MILLISECONDS = 30000;

        public const int NO_TIMEOUT = 0;
        #endregion

        #region override

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("MessageType", _messageType.Value, true),
                writer.CreateAttributeSerializer("Message", _message, true),
                writer.CreateAttributeSerializer("NotificationType", _notificationType, true),
                writer.CreateAttributeSerializer("Timeout", _timeout, true)
                );
        }

        /// <summary>
        /// Sorts errors before everything else and treats all other pairs as equal. List.Sort is
        /// not stable, so the order among equal entries is not kept.
        /// </summary>
        public int CompareTo(SystemNotificationInfo other)
        {
            // if this is an error, and the other is not, this is "bigger" (show this first)
            if (_notificationType == NotificationTypeEnum.Error && other._notificationType != NotificationTypeEnum.Error)
            {
                return -1;
            }

            // if this is not an error, and the other is, the other is larger
            if (_notificationType != NotificationTypeEnum.Error && other._notificationType == NotificationTypeEnum.Error)
            {
                return 1;
            }

            // if they are both errors, or none of the is an error, they are equal
            return 0;
        }
        #endregion override
    }
}
