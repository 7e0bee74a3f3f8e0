using System;

namespace PellaLor.Common.Policy.PolicyAction
{
    /// <summary>
    /// Values shared by the policy actions (the common ones and the Exchange edition's MoveToFolder).
    /// </summary>
    public static class PolicyActionCommonConfiguration
    {
        /// <summary>
        /// The module the update manager updates for the policy actions. The actions keep no data
        /// that an update brings (no definitions, no engines), so it is Guid.Empty: no update is
        /// requested.
        /// </summary>
        public static Guid UPDATE_MODULE_GUID
        {
            get { return Guid.Empty; }
        }
    }
}
