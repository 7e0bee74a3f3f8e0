/*
 * Defines the toolbar client kinds and its update, synchronization and settings-ownership options.
 * Every enum starts at 1, so a zero value matches no named member.
 */
using PellaLor.Common;
using PellaLor.Common.Core;

using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService
{
    public enum ToolbarTypeEnum
    {
        OWA = 1,
        Outlook = 2
    }

    public enum ToolbarClientUpdateTypeEnum
    {
        AskFirst = 1,
        UpdateAutomatically = 2,
        NeverUpdate = 3,
        DialogWithProgressIndicator = 4
    }

    /// <summary>
    /// Values are ordinal codes, not minutes: Every_10_Minutes is 2 and Daily is 7.
    /// </summary>
    public enum ToolbarClientSynchronizationTypeEnum
    {
        NeverSynchronize = 1,
        Every_10_Minutes = 2,
        Every_20_Minutes = 3,
        Every_30_Minutes = 4,
        Every_Hour = 5,
        Every_2_Hours = 6,
        Daily = 7,
    }

    public enum ToolbarClientPrimaryOwnerOfSettingsEnum
    {
        Toolbar = 1,
        Server = 2,
    }
}
