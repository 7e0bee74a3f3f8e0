/*
 * Defines the internal-mail variant of the move-to-folder policy action, identified by its own
 * module GUID and by the Internal mail direction.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Internal
{
    public sealed class MoveToFolderPolicyAction : MoveToFolderPolicyActionBase
    {
        /// <summary>
        /// The same GUID string is passed to the information provider below and appears in the
        /// dialog's ModuleGuids, so all three must be changed together.
        /// </summary>
        public static Guid MODULEGUID = new Guid(@"{9B490B5A-5D1B-4AF3-96DB-9F8EFFECB7B9}");

        /// <summary>
        /// Runs once for this type, apart from the identical call in the Inbound class's static
        /// constructor.
        /// </summary>
        static MoveToFolderPolicyAction()
        {
            RegisterMoveToFolderPolicyActionRetentionChecker();
        }

        public MoveToFolderPolicyAction()
            : base(new MoveToFolderPolicyActionInformationProvider(MailDirectionEnum.Internal, @"{9B490B5A-5D1B-4AF3-96DB-9F8EFFECB7B9}"))
        {
        }

        public override Guid ModuleGUID
        {
            get
            {
                return MODULEGUID;
            }
        }
    } // end of sealed class MoveToFolderPolicyAction : MoveToFolderPolicyActionBase
} // end of namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Internal
