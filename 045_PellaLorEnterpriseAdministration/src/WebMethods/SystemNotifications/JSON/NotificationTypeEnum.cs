namespace PellaLor.Enterprise.Administration.WebMethods.SystemNotifications.JSON
{
    /// <summary>
    /// These numbers are sent to the client as NotificationType.
    /// </summary>
    public enum NotificationTypeEnum
    {
        Alert = 1,
        Success = 2,
        Error = 3,
        Warning = 4,
        Information = 5,
        Confirm = 6,

        /// <summary>
        /// The name the Mail Gateway's site gives Alert, the gravest type (missing or failing
        /// connectors, as a blocked installation), kept apart from Error.
        /// </summary>
        Critical = Alert,
        // the name the Exchange edition's site gives its notice of an available Exchange update
        UpdateAvailable = Information
    }
}
