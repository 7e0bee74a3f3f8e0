/*
 * Defines the inbound variant of the move-to-folder policy action, identified by its own module
 * GUID and by the Inbound mail direction.
 */
namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Inbound
{
	using System;
	using PellaLor.Common.Plugin.v1;

    public sealed class MoveToFolderPolicyAction : MoveToFolderPolicyActionBase
    {
        /// <summary>
        /// The same GUID string is passed to the information provider below and appears in the
        /// dialog's ModuleGuids, so all three must be changed together.
        /// </summary>
        public static Guid MODULEGUID = new Guid(@"{D6DCC53D-D22B-4b3e-9BE2-A021F852F344}");

        /// <summary>
        /// A static constructor runs once per type, before the first instance is created or the
        /// first static member is read.
        /// </summary>
        static MoveToFolderPolicyAction()
        {
            RegisterMoveToFolderPolicyActionRetentionChecker();
        }

        public MoveToFolderPolicyAction()
            : base(new MoveToFolderPolicyActionInformationProvider(MailDirectionEnum.Inbound, @"{D6DCC53D-D22B-4b3e-9BE2-A021F852F344}"))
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
} // end of namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Inbound
