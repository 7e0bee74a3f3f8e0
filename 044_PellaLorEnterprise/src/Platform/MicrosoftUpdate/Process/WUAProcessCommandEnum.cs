/*
 * WUA process command codes: 1 to 4, then ErrorOccurred at 9; none equals zero.
 */
namespace PellaLor.Enterprise.Platform.MicrosoftUpdate.Process
{
    internal enum WUAProcessCommandEnum
    {
        GetUpdateList = 1,
        IsMicrosoftUpdateSupported = 2,
        GetIsMicrosoftUpdateEnabled = 3,
        SetIsMicrosoftUpdateEnabled = 4,
        ErrorOccurred = 9
    }
}
