namespace PellaLor.SMTP.Administration.Controls.Webservices.v1
{
    /// <summary>
    /// The notifications the notification web service subscribes an address to: the important information of its
    /// user group, as the hosted trial subscribes a new customer's contact (the SMTP edition's NotificationTypeEnum).
    /// </summary>
    internal enum WebServiceEventsEnum : ushort
    {
        NotificationEvent = PellaLor.SMTP.Data.NotificationTypeEnum.ImportantInformation
    }

    /// <summary>
    /// The priority the user group web service gives the steps it writes into the service's activity log (which logs
    /// every step alike).
    /// </summary>
    internal static class LoggingTypes
    {
        internal const int prioHigh = 1;
    }
}
