using System;
using System.Runtime.Serialization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Policy.PolicyAction.AddHeader
{
	/// <summary>
	/// An information provider for a policy action plugin that allows an e-mail header to be appended.
	/// </summary>
	[Serializable]
	public sealed class AddHeaderPolicyActionInformationProvider : PolicyActionInformationProviderBase
	{
		#region Constants

		/// <summary>
		/// A constant specifying the default policy action order.
		/// </summary>
		internal const int DEFAULT_ACTION_ORDER = 2000;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new empty instance of the <see cref="PolicyActionInformationProviderBase"/> class.
		/// </summary>
		public AddHeaderPolicyActionInformationProvider()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PolicyActionInformationProviderBase"/> class.
		/// </summary>
		/// <param name="mailDirection">The mail direction the policy action is supported in.</param>
		/// <param name="policyActionGuid">The GUID of the policy action.</param>
		internal AddHeaderPolicyActionInformationProvider(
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
		internal AddHeaderPolicyActionInformationProvider(
			Plugin.v1.MailDirectionEnum mailDirection,
			Guid policyActionGuid)
			: base(mailDirection, policyActionGuid)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PolicyActionInformationProviderBase"/> class.
		/// </summary>
		/// <param name="reader">A reader to read the serialized data from.</param>
		public AddHeaderPolicyActionInformationProvider(SerializationReader reader)
			: base(reader)
		{
		}

#if !COMPACTFRAMEWORK
		/// <summary>
		/// Initializes a new instance of the <see cref="PolicyActionInformationProviderBase"/> class.
		/// </summary>
		/// <param name="info">The information.</param>
		/// <param name="context">The context.</param>
		private AddHeaderPolicyActionInformationProvider(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
#endif

		#endregion

		#region Overrides of PolicyActionInformationProviderBase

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
		/// Returns the title of the policy action.
		/// </summary>
		/// <param name="languageID">An integer used to ensure strings are displayed in the proper language.</param>
		/// <returns>A string specifying the title of the policy action.</returns>
		public override string GetPolicyActionTitle(int languageID)
		{
			return AddHeaderPolicyActionTextResource.GetText(languageID, AddHeaderPolicyActionTextResource.TextIDModuleFullName);
		}

		/// <summary>
		/// Returns the public information about them module.
		/// </summary>
		/// <param name="languageID">An integer used to ensure strings are displayed in the proper language.</param>
		/// <returns>Public information about them module.</returns>
		public override string GetPolicyActionDescription(int languageID)
		{
			return AddHeaderPolicyActionTextResource.GetText(languageID, AddHeaderPolicyActionTextResource.TextIDModuleDescription);
		}

		/// <summary>
		/// Creates the default settings for the policy action.
		/// </summary>
		/// <param name="policyActionType">The type of policy action to create the default settings for.</param>
		/// <returns>Default settings for the policy action or <see langword="null"/> if the module does not support settings.</returns>
		public override IPolicyActionSettings CreateDefaultSettings(PolicyActionTypeEnum policyActionType)
		{
			bool isClassify = (PolicyActionTypeEnum.Classify == policyActionType);
			return new AddHeaderPolicyActionSettings
				{
					HeaderValue = isClassify ? "E-mail accepted (%reason%)" : "E-mail blocked (%reason%)",
				};
		}

		#endregion

		/// <summary>
		/// The action's administration control.
		/// </summary>
		public override System.Type WebAdministration
		{
			get { return typeof(AddHeaderPolicyActionAdminstration); }
		}
	}
}
