using System;

namespace PellaLor.Exchange.Administration.WebMethods.SystemNotifications.JSON
{
    /// <summary>
    /// Message Type Enum
    /// </summary>
    internal sealed class ExchangeMessageTypeEnum : Enterprise.Administration.WebMethods.SystemNotifications.JSON.EnterpriseMessageTypeEnum
    {
        /// <summary>
        /// Constructor for message type enumerator
        /// </summary>
        /// <param name="value">Integer value</param>
        ExchangeMessageTypeEnum(int value) :
            base(value)
        {
        }
    }
}
