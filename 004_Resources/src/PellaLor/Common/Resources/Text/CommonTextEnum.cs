using System;

namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The common phrases (CommonPhrases) under the names the SMTP edition's site (018) gives them: its buttons, the
    /// states of the service that its status callback reports, and its user group dialog's tab.
    /// </summary>
    public enum CommonTextEnum
    {
        ButtonSaveChangesText = CommonPhrases.Save,
        ButtonCancelCaption = CommonPhrases.Cancel,
        ServiceStatusRunning = 18,
        ServiceStatusStopped = 19,
        ServiceStatusContinuePending = 63,
        ServiceStatusPaused = 64,
        ServiceStatusPausePending = 65,
        ServiceStatusStartPending = 66,
        ServiceStatusStopPending = 67,
        InformationAdministrationServiceDown = 476,
        InformationServiceDown = 477,
        InformationGlobalAdministration = 478
    }
}
