/*
 * Shared behaviour of the three direction-specific delete actions: Enabled is always true, the
 * order comes from the information provider's constant, no settings are loaded, and every
 * transaction gets the delete-email result. Subclasses add only their direction, provider and
 * module GUID.
 */
using System;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.PolicyAction.Delete
{
	public abstract class DeletePolicyActionBase : PolicyAction
	{
		/// <summary>
		/// A single group GUID shared by the inbound, internal and outbound subclasses.
		/// </summary>
		private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{673216C9-5559-4CD4-A28B-D42756C4607D}");


		protected DeletePolicyActionBase(DeletePolicyActionInformationProvider informationProvider)
			: base(informationProvider)
		{
		}

		#region Overrides

		#region Internal

		public override Guid PolicyPluginGroupGuid
		{
			get
			{
				return POLICY_PLUGIN_GROUP_GUID;
			}
		}

		/// <summary>
		/// Nothing to load, because DeletePolicyActionSettings holds no values.
		/// </summary>
		protected override void LoadSettingsCallback(IPolicyActionSettings settings)
		{
		}

		#endregion

		#region Public

		public override Guid UpdateModuleGUID
		{
			get
			{
				return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID;
			}
		}

		public override int ActionOrder
		{
			get
			{
				return DeletePolicyActionInformationProvider.DEFAULT_ACTION_ORDER;
			}
		}

		public override bool Enabled
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Does not look at user or transaction; every mail gets the same constant result.
		/// </summary>
		protected override PolicyActionApplyActionResult ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
		{
			return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_DELETE_EMAIL;
		}

		public override bool PluginAdmin
		{
			get { return true; }
		}

		public override string GetModuleDescription(int languageID)
		{
			return DeletePolicyActionTextResource.GetText(
				languageID,
				DeletePolicyActionTextResource.TextIDModuleDescription);
		}

		public override string GetModuleFullName(int languageID)
		{
			return DeletePolicyActionTextResource.GetText(
				languageID,
				DeletePolicyActionTextResource.TextIDModuleFullName);
		}

		#endregion

		#endregion
	}
}
