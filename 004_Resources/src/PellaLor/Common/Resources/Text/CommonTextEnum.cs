using System;

namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The common phrases (CommonPhrases) under the names the SMTP edition's site gives them: its buttons, the
    /// states of the service that its status callback reports, and its user group dialog's tab.
    /// </summary>
    public enum CommonTextEnum
    {
        ButtonSaveChangesText = CommonPhrases.Save,
        ButtonCancelCaption = CommonPhrases.Cancel,
        ServiceStatusRunning = CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusRunning,
        ServiceStatusStopped = CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusStopped,
        ServiceStatusContinuePending = CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusContinuePending,
        ServiceStatusPaused = CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusPaused,
        ServiceStatusPausePending = CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusPausePending,
        ServiceStatusStartPending = CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusStartPending,
        ServiceStatusStopPending = CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusStopPending,
        InformationAdministrationServiceDown = 476,
        InformationServiceDown = 477,
        InformationGlobalAdministration = 478
    }
}
