using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Policy.PolicyAction.BlockedDelivery
{
	/// <summary>
	/// An information provider for a policy action plugin that blocks delivery of e-mail.
	/// </summary>
	[Serializable]
	public sealed class BlockedDeliveryPolicyActionInformationProvider : PolicyActionInformationProviderBase
	{
		#region Constants

		/// <summary>
		/// A constant specifying the default policy action order.
		/// </summary>
		internal const int DEFAULT_ACTION_ORDER = 999;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new empty instance of the <see cref="PolicyActionInformationProviderBase"/> class.
		/// </summary>
		public BlockedDeliveryPolicyActionInformationProvider()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PolicyActionInformationProviderBase"/> class.
		/// </summary>
		/// <param name="mailDirection">The mail direction the policy action is supported in.</param>
		/// <param name="policyActionGuid">The GUID of the policy action.</param>
		internal BlockedDeliveryPolicyActionInformationProvider(
			Plugin.v1.MailDirectionEnum mailDirection,
			string policyActionGuid)
			: base(mailDirection, policyActionGuid)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PolicyActionInformationProviderBase"/> class.
		/// </summary>
		/// <param name="mailDirection">The mail direction the policy action is supported in.</param>
		/// <param name="policyActionGuid">The GUID of the policy action.</param>
		internal BlockedDeliveryPolicyActionInformationProvider(
			Plugin.v1.MailDirectionEnum mailDirection,
			Guid policyActionGuid)
			: base(mailDirection, policyActionGuid)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PolicyActionInformationProviderBase"/> class.
		/// </summary>
		/// <param name="reader">A reader to read the serialized data from.</param>
		public BlockedDeliveryPolicyActionInformationProvider(SerializationReader reader)
			: base(reader)
		{
		}

#if !COMPACTFRAMEWORK
		/// <summary>
		/// Initializes a new instance of the <see cref="PolicyActionInformationProviderBase"/> class.
		/// </summary>
		/// <param name="info">The information.</param>
		/// <param name="context">The context.</param>
		private BlockedDeliveryPolicyActionInformationProvider(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
#endif

		#endregion

		#region Overrides of PolicyActionInformationProviderBase

		/// <summary>
		/// Determines whether the policy provider plugin supports the specified policy action type.
		/// </summary>
		/// <param name="policyActionType">Type of the policy action.</param>
		public override bool SupportsPolicyActionType(PolicyActionTypeEnum policyActionType)
		{
			return (policyActionType == PolicyActionTypeEnum.Block);
		}

		/// <summary>
		/// Returns the default policy action order this policy action should be ordered at default, when it is
		/// added to a policy.
		/// </summary>
		public override int DefaultPolicyActionOrder
		{
			get
			{
				return DEFAULT_ACTION_ORDER;
			}
		}

		/// <summary>
		/// Gets the policy action title.
		/// </summary>
		/// <param name="languageID">An integer used to ensure strings are displayed in the proper language.</param>
		/// <returns>
		/// A string specifying the title of the policy action.
		/// </returns>
		public override string GetPolicyActionTitle(int languageID)
		{
			return BlockedDeliveryPolicyActionTextResource.GetText(languageID, 0);
		}

		/// <summary>
		/// Gets the policy action description.
		/// </summary>
		/// <param name="languageID">An integer used to ensure strings are displayed in the proper language.</param>
		/// <returns>
		/// Public information about them module.
		/// </returns>
		public override string GetPolicyActionDescription(int languageID)
		{
			return BlockedDeliveryPolicyActionTextResource.GetText(languageID, 1);
		}

		/// <summary>
		/// Creates the default settings for the policy action.
		/// </summary>
		/// <param name="policyActionType">The type of policy action to create the default settings for.</param>
		/// <returns>Default settings for the policy action or <see langword="null"/> if the module does not support settings.</returns>
		public override IPolicyActionSettings CreateDefaultSettings(
			PolicyActionTypeEnum policyActionType)
		{
			return BlockedDeliveryPolicyActionSettings.CreateDefaultSettings(SupportedMailDirection);
		}

		#endregion

		/// <summary>
		/// The action's administration control.
		/// </summary>
		public override System.Type WebAdministration
		{
			get { return (SupportedMailDirection == Plugin.v1.MailDirectionEnum.InternalMail) ? typeof(Internal.BlockedDeliveryPolicyActionAdministration) : typeof(Outbound.BlockedDeliveryPolicyActionAdministration); }
		}
	}
}
