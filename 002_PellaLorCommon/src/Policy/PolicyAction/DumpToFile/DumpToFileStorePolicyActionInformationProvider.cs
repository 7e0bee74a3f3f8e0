/*
 * Describes the dump-to-file action to the policy framework. Its title and description come from
 * DumpToFileStoreTextResource, its default order is 1000, it reports itself supported by the
 * solution, its default settings have an empty path, and its control is
 * DumpToFileStorePolicyActionAdministration. Unlike the delete provider, it does not override
 * MutuallyExclusivePolicyActionGuids.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Policy.PolicyAction.DumpToFile;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Policy.PolicyAction.DumpToFile
{
	[Serializable]
	public sealed class DumpToFileStorePolicyActionInformationProvider : PolicyActionInformationProviderBase
	{
		/// <summary>
		/// DumpToFileStorePolicyActionBase.ActionOrder returns this same value, which is lower than
		/// the delete provider's 7000.
		/// </summary>
		internal const int DEFAULT_ACTION_ORDER = 1000;

		#region Constructors

		public DumpToFileStorePolicyActionInformationProvider()
		{
		}

		internal DumpToFileStorePolicyActionInformationProvider(MailDirectionEnum mailDirection, string policyActionGuid)
			: base(mailDirection, policyActionGuid)
		{
		}

		internal DumpToFileStorePolicyActionInformationProvider(MailDirectionEnum mailDirection, Guid policyActionGuid)
			: base(mailDirection, policyActionGuid)
		{
		}

		/// <summary>
		/// The deserialization constructors defer entirely to the base, since this class adds no
		/// fields.
		/// </summary>
		public DumpToFileStorePolicyActionInformationProvider(SerializationReader reader) : base(reader)
		{
		}

		private DumpToFileStorePolicyActionInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context)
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

		public override bool SupportedBySolution
		{
			get
			{
				return true;
			}
		}

		public override string GetPolicyActionTitle(int languageID)
		{
			return DumpToFileStoreTextResource.GetText(languageID,
				DumpToFileStoreTextResource.TextIDModuleFullName);
		}

		public override string GetPolicyActionDescription(int languageID)
		{
			return DumpToFileStoreTextResource.GetText(languageID,
				DumpToFileStoreTextResource.TextIDModuleDescription);
		}

		/// <summary>
		/// The new settings have an empty DumpPath, so they fail Validate until a path is entered.
		/// </summary>
		public override IPolicyActionSettings CreateDefaultSettings(PolicyActionTypeEnum policyActionType)
		{
			return new DumpToFileStorePolicyActionSettings();
		}

		#endregion

		/// <summary>
		/// The action's administration control.
		/// </summary>
		public override System.Type WebAdministration
		{
			get { return typeof(DumpToFileStorePolicyActionAdministration); }
		}
	}
}
