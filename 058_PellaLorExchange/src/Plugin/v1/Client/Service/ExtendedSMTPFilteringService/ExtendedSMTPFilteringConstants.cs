/*
 * Defines the heuristics level, from Off at 0 up to High at 2, and a flags enum of combinable user
 * states.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Core;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService
{
    internal enum ExtendedSMTPFilteringHeuristicsEnum : byte
    {
        Off = 0,
        Normal = 1,
        High = 2
    }

    /// <summary>
    /// Each member is its own bit, for example FilterEnabled | AntivirusEnabled = 2 + 4 = 6;
    /// Unknown (0) means no bit is set.
    /// </summary>
    [Flags]
    internal enum ExtendedSMTPFilteringIntelligentRoutingUserStateEnum
    {
        Unknown = 0,
        AllUsers = 1 << 0,
        FilterEnabled = 1 << 1,
        AntivirusEnabled = 1 << 2,
        EmailEnabledGroups = 1 << 3,
        OnlyMarkedMailboxes = 1 << 4
    }
}
