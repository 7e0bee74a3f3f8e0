using System.Collections.Generic;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Policy.PolicyAction
{
    /// <summary>
    /// Collects the mail changes that the policy actions of one mail ask for (signatures, subject
    /// prefixes, blocked delivery …) while the actions of all its recipients run, and makes them
    /// once afterwards: handlers that can be joined are joined, so a change asked for by the
    /// actions of several recipients is made once.
    /// </summary>
    public sealed class PolicyActionPostProcessingEmailManipulationManager : ReferenceCounter, IPolicyActionPostProcessingEmailManipulationManager
    {
        private readonly List<IPolicyActionPostProcessingEmailManipulationHandler> _handlers = new List<IPolicyActionPostProcessingEmailManipulationHandler>();

        /// <summary>
        /// Adds the mail change of an action's result, joining it to an earlier one where it can be.
        /// </summary>
        public void Add(PolicyActionApplyActionResult policyActionResult)
        {
            IPolicyActionPostProcessingEmailManipulationHandler handler = policyActionResult == null ? null : policyActionResult.PostProcessingEmailManipulationHandler;
            if (handler == null)
                return;

            foreach (IPolicyActionPostProcessingEmailManipulationHandler existing in _handlers)
            {
                if (existing.TryConcat(handler))
                    return;
            }

            _handlers.Add(handler);
        }

        /// <summary>
        /// Makes the collected mail changes, in the order they were added.
        /// </summary>
        /// <param name="deleteMail">Whether a change asks for the mail to be deleted.</param>
        public void Apply(out bool deleteMail)
        {
            deleteMail = false;
            foreach (IPolicyActionPostProcessingEmailManipulationHandler handler in _handlers)
            {
                bool delete;
                handler.Apply(out delete);
                deleteMail |= delete;
            }

            _handlers.Clear();
        }

        public void ReleasedToPool()
        {
            _handlers.Clear();
        }

        protected override void DisposeReference(bool disposing)
        {
            _handlers.Clear();
        }
    }
}
