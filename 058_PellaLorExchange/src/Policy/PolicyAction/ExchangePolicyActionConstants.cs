/*
 * Holds two ordering numbers for policy actions: 5999 for move-to-folder and 500 for redelegation.
 */
using System;

namespace PellaLor.Exchange.Policy.PolicyAction
{
    internal static class ExchangePolicyActionConstants
    {
        internal const Int32 MoveToFolderPolicyActionOrder = 5999;

        internal const Int32 RedelegateToOtherUserOrder = 500;
    }
}
