/*
 * Describes the delete action to the policy framework. Its title and description come from
 * DeletePolicyActionTextResource, its default order is 7000, its default settings are an empty
 * DeletePolicyActionSettings and its control is DeletePolicyActionAdministration. The mail
 * direction given at construction decides which other actions it excludes.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Policy.PolicyAction.Delete
{
	[Serializable]
	public sealed class DeletePolicyActionInformationProvider : PolicyActionInformationProviderBase
	{
		/// <summary>
		/// DeletePolicyActionBase.ActionOrder returns this same constant, so the action's order and
		/// the provider's default always agree.
		/// </summary>
		internal const int DEFAULT_ACTION_ORDER = 7000;

		#region Constructors

		public DeletePolicyActionInformationProvider()
		{
		}

		internal DeletePolicyActionInformationProvider(MailDirectionEnum mailDirection, string policyActionGuid)
			: base(mailDirection, policyActionGuid)
		{
		}

		internal DeletePolicyActionInformationProvider(MailDirectionEnum mailDirection, Guid policyActionGuid)
			: base(mailDirection, policyActionGuid)
		{
		}

		/// <summary>
		/// The reader and SerializationInfo constructors leave restoring to the base, since this
		/// class adds no fields.
		/// </summary>
		public DeletePolicyActionInformationProvider(SerializationReader reader) : base(reader)
		{
		}

		private DeletePolicyActionInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		#region Overrides

		public override int DefaultPolicyActionOrder
		{
			get
			{
				return DEFAULT_ACTION_ORDER;
			}
		}

		public override Guid[] MutuallyExclusivePolicyActionGuids
		{
			get
			{
				// Inbound and Internal each get two GUIDs. Any other direction, Outbound included,
				// falls through to null rather than an empty array, so callers must handle null.
				MailDirectionEnum mailDirection = SupportedMailDirection;
				switch (mailDirection)
				{
					case MailDirectionEnum.Inbound:
						return new Guid[]
							{
								new Guid(@"{D6DCC53D-D22B-4b3e-9BE2-A021F852F344}"),   // BounceExistingEmailPolicyAction
								new Guid(@"{724CF6BF-06F9-4398-A31F-493E39B0927F}"),   // TarpitPolicyAction
							};
					case MailDirectionEnum.Internal:
						return new Guid[]
							{
								new Guid(@"{9B490B5A-5D1B-4AF3-96DB-9F8EFFECB7B9}"),   // QuarantinePolicyAction
								new Guid(@"{61871871-6795-4E5E-BFBB-C3D4F62E51D7}"),   // ForwardAsPolicyAction
							};
				}

				return null;
			}
		}

		public override string GetPolicyActionTitle(int languageID)
		{
			return DeletePolicyActionTextResource.GetText(
				languageID,
				DeletePolicyActionTextResource.TextIDModuleFullName);
		}

		public override string GetPolicyActionDescription(int languageID)
		{
			return DeletePolicyActionTextResource.GetText(
				languageID,
				DeletePolicyActionTextResource.TextIDModuleDescription);
		}

		/// <summary>
		/// policyActionType is ignored; every type gets the same empty settings object.
		/// </summary>
		public override IPolicyActionSettings CreateDefaultSettings(PolicyActionTypeEnum policyActionType)
		{
			return new DeletePolicyActionSettings();
		}

		#endregion

		/// <summary>
		/// The action's administration control.
		/// </summary>
		public override System.Type WebAdministration
		{
			get { return typeof(DeletePolicyActionAdministration); }
		}
	}
}
