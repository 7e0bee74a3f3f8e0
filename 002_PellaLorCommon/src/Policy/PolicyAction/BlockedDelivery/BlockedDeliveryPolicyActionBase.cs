using System;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.PolicyAction.BlockedDelivery
{
	/// <summary>
	/// A policy action that blocks delivery of e-mail.
	/// </summary>
	public abstract class BlockedDeliveryPolicyActionBase : PolicyAction
	{
		#region Constants

		/// <summary>
		/// A constant specifying the GUID of the Common Policy Actions plugin group.
		/// </summary>
		private static readonly Guid POLICY_PLUGIN_GROUP_GUID =
			new Guid("{26D47438-668B-4ACD-BA00-38A774609C46}");

		#endregion

		#region Private member variables

		/// <summary>
		/// Defines the policy action result.
		/// </summary>
		private PolicyActionApplyActionResultEnum _policyActionResult =
			PolicyActionApplyActionResultEnum.MainActionAppliedStopCurrentPolicyCollection;

		/// <summary>
		/// A reference to the settings.
		/// </summary>
		private BlockedDeliveryPolicyActionSettings _settings = new BlockedDeliveryPolicyActionSettings();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BlockedDeliveryPolicyActionBase"/> class.
		/// </summary>
		/// <param name="informationProvider">The information provider.</param>
		protected BlockedDeliveryPolicyActionBase(BlockedDeliveryPolicyActionInformationProvider informationProvider)
			: base(informationProvider)
		{
		}

		#endregion

		#region Overrides of PolicyAction

		/// <summary>
		/// Gets or sets the GUID of the policy plugin group this policy action belongs to (if supported by the plugin).
		/// </summary>
		/// <value></value>
		public override Guid PolicyPluginGroupGuid
		{
			get
			{
				return POLICY_PLUGIN_GROUP_GUID;
			}
		}

		/// <summary>
		/// Loads the settings callback.
		/// </summary>
		/// <param name="settings">The settings.</param>
		protected override void LoadSettingsCallback(IPolicyActionSettings settings)
		{
			LoadSettingsCallback(settings as BlockedDeliveryPolicyActionSettings);
		}

		/// <summary>
		/// Loads the settings callback.
		/// </summary>
		/// <param name="settings">The settings.</param>
		private void LoadSettingsCallback(BlockedDeliveryPolicyActionSettings settings)
		{
			if (null != settings)
			{
				_settings = settings;
				// Deleting blocked mail also stops the rest of the current policy collection;
				// otherwise later actions still run.
				_policyActionResult
					= _settings.DeleteEmail
						  ? PolicyActionApplyActionResultEnum.
						  	MainActionAppliedStopCurrentPolicyCollection
						  : PolicyActionApplyActionResultEnum.MainActionApplied;
			}
		}

		/// <summary>
		/// Gets the GUID of the shared update module the extension module belongs to. This must be a unique identifier			
		/// and must be equal to the GUID of any other module the extension module requires to be updated simultaneously
		/// (as a module package).
		/// </summary>
		/// <value></value>
		public override Guid UpdateModuleGUID
		{
			get
			{
				return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID;
			}
		}

		/// <summary>
		/// Gets the policy action order of the policy action. The policy actions are executed in ascending order.
		/// </summary>
		/// <value></value>
		public override int ActionOrder
		{
			get
			{
				return BlockedDeliveryPolicyActionInformationProvider.DEFAULT_ACTION_ORDER;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the policy action is enabled.
		/// </summary>
		/// <value></value>
		public override bool Enabled
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Applies the action callback.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="transaction">The transaction.</param>
		protected override PolicyActionApplyActionResult ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
		{
			IPluginUser sender = GetSenderUser(user, transaction);
			BlockDeliveryPolicyActionPostProcessingEmailManipulationHandler actionManipulationHandler =
				new BlockDeliveryPolicyActionPostProcessingEmailManipulationHandler(sender, transaction.Mail.Subject, transaction.MailTo[0], transaction.FilterResult.Reason, PluginHost);
			return new PolicyActionApplyActionResult(_policyActionResult, actionManipulationHandler);
		}

		/// <summary>
		/// Returns the information about them module.
		/// </summary>
		/// <param name="languageID">An integer used to ensure strings are displayed in the proper language.</param>
		/// <returns>Information about them module.</returns>
		public override string GetModuleDescription(int languageID)
		{
			// Uses text 1 both here and for the full name below, so the description and the name
			// are the same text.
			return BlockedDeliveryPolicyActionTextResource.GetText(languageID, 1);
		}

		/// <summary>
		/// Returns the full name of the module.
		/// </summary>
		/// <param name="languageID">An integer used to ensure strings are displayed in the proper language.</param>
		/// <returns>A string representing the full name of the module.</returns>
		public override string GetModuleFullName(int languageID)
		{
			return BlockedDeliveryPolicyActionTextResource.GetText(languageID, 1);
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Returns the sender IPluginUser object.
		/// </summary>
		/// <param name="user">The IPluginUser object based on the filter result user id.</param>
		/// <param name="transaction">The transaction.</param>
		/// <returns></returns>
		protected abstract IPluginUser GetSenderUser(IPluginUser user, IMailTransaction transaction);

		#endregion
	}
}
