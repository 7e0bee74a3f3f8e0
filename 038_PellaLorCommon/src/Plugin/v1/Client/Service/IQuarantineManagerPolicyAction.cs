/*
 * A policy action that returns an interface for working with quarantined mail.
 */
#region Imports

using PellaLor.Common.Policy.PolicyAction;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Service
{
    public interface IQuarantineManagerPolicyAction : IPolicyAction
    {
        IQuarantineManagerInteraction GetQuarantineManager();
    }
}
