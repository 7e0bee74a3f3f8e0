using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Policy.PolicyAction
{
    /// <summary>
    /// The post-processing manager of a mail whose changes are not made (a mail that is blocked
    /// outright): it takes the changes the actions ask for and makes none.
    /// </summary>
    public sealed class NullPolicyActionPostProcessingEmailManipulationManager : ReferenceCounter, IPolicyActionPostProcessingEmailManipulationManager
    {
        /// <summary>
        /// The one instance.
        /// </summary>
        public static readonly NullPolicyActionPostProcessingEmailManipulationManager Instance = new NullPolicyActionPostProcessingEmailManipulationManager();

        private NullPolicyActionPostProcessingEmailManipulationManager()
        {
        }

        public void Add(PolicyActionApplyActionResult policyActionResult)
        {
        }

        public void Apply(out bool deleteMail)
        {
            deleteMail = false;
        }

        public void ReleasedToPool()
        {
        }

        protected override void DisposeReference(bool disposing)
        {
        }
    }
}
