using System;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager
{
    /// <summary>
    /// Flags in a byte, so notification types can be combined. Nothing means no notifications at
    /// all.
    /// </summary>
    [Flags]
    public enum NotificationTypeEnum : byte
    {
        Nothing = 0,
        DailyStatistics = 1,
        WeeklyStatistics = 2,
        MonthlyStatistics = 4,
        UpdateAvailable = 8,
        ImportantInformation = 16,
        LatestNews = 32,
        QuarantinedEmailCount = 64,
        SystemDiagnostics = 128,

        /// <summary>
        /// The names the administration's notifications grid gives <see cref="Nothing"/> and <see cref="QuarantinedEmailCount"/>
        /// </summary>
        None = Nothing,
        QuarantineCount = QuarantinedEmailCount,

        /// <summary>
        /// The usergroup column of the administration's notifications grid: it holds the entry's usergroup, no notification type,
        /// so it names no flag (<see cref="Nothing"/>) and its entries sort as equal
        /// </summary>
        Usergroup = Nothing,

        /// <summary>
        /// The name the Mail Gateway's hosted trial gives the notice it registers for the contact of a new trial
        /// usergroup: the licence information of <see cref="ImportantInformation"/>.
        /// </summary>
        LicenseApproaching = ImportantInformation,
        // the names the Exchange edition's upgrade (RunOnce) gives the immediate notices about its directory's users
        Immediate_UserAdded = ImportantInformation,
        Immediate_UserDeleted = ImportantInformation,
        Immediate_UserRestored = ImportantInformation,
        Immediate_UserDisabled = ImportantInformation,
        Immediate_UserEnabled = ImportantInformation
    }
}
