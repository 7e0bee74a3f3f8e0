using System;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.PolicyAction.AddHeader
{
	/// <summary>
	/// A policy action that allows an e-mail header to be added to the processed e-mail.
	/// </summary>
	public abstract class AddHeaderPolicyActionBase : PolicyAction
	{
		#region Constants

		/// <summary>
		/// A constant specifying the GUID of the policy plugin group.
		/// </summary>
		private static readonly Guid POLICY_PLUGIN_GROUP_GUID =
			new Guid("{2AB47200-7FC2-48B3-92EF-9E1B7AE032BD}");

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PolicyAction"/> class.
		/// </summary>
		/// <param name="informationProvider">The information provider.</param>
		protected AddHeaderPolicyActionBase(AddHeaderPolicyActionInformationProvider informationProvider)
			: base(informationProvider)
		{
		}

		#endregion

		#region Protected properties

		/// <summary>
		/// Gets the value of the header added to each e-mail indicating the processing direction.
		/// </summary>
		protected abstract string MailDirectionHeaderValue
		{
			get;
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
		/// Replaced only when a settings object of this exact type is loaded; until then a default
		/// instance is used, whose header value is empty.
		/// </summary>
		private AddHeaderPolicyActionSettings _settings = new AddHeaderPolicyActionSettings();
		/// <summary>
		/// Loads the settings callback.
		/// </summary>
		/// <param name="settings">The settings.</param>
		protected override void LoadSettingsCallback(IPolicyActionSettings settings)
		{
			// A settings object of another type becomes null through the cast and is ignored, so
			// the previous settings stay in force.
			LoadSettingsCallback(settings as AddHeaderPolicyActionSettings);
		}

		/// <summary>
		/// Loads the settings callback.
		/// </summary>
		/// <param name="settings">The settings.</param>
		private void LoadSettingsCallback(AddHeaderPolicyActionSettings settings)
		{
			if (null != settings)
			{
				_settings = settings;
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
				return AddHeaderPolicyActionInformationProvider.DEFAULT_ACTION_ORDER;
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
		protected override PolicyActionApplyActionResult ApplyActionCallback(
			IPluginUser user,
			IMailTransaction transaction)
		{
			MailHeaderCollection headers = transaction.Mail.AllHeaders;
			// Only the literal placeholder %reason% is replaced; with the empty default header
			// value the header is still added, with an empty value.
			headers.Add(new MailHeaderItem(_settings.HeaderName, _settings.HeaderValue.Replace("%reason%", transaction.FilterResult.Reason)));
			// This header name is fixed here and does not follow the settings, so renaming the
			// result header leaves the direction header unchanged.
			headers.Add(new MailHeaderItem("X-PellaLor-Direction", MailDirectionHeaderValue));
			if (_settings.ApplyFilterHeaders)
			{
				foreach (MailHeaderItem item in transaction.FilterResultMailHeaders)
				{
					// The same header item is now also held by the filter result collection, so
					// its reference count is raised before it is shared with the mail.
					item.AddReference();
					headers.Add(item);
				}
			}
			// Headers are added on every call; nothing stops a header from being added twice if
			// the action runs again on the same mail.
			return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_APPLIED;
		}

		/// <summary>
		/// Gets a value indicating whether the module is an administrative plugin.
		/// </summary>
		public override bool PluginAdmin
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns the information about them module.
		/// </summary>
		/// <param name="languageID">An integer used to ensure strings are displayed in the proper language.</param>
		/// <returns>Information about them module.</returns>
		public override string GetModuleDescription(int languageID)
		{
			return AddHeaderPolicyActionTextResource.GetText(languageID, AddHeaderPolicyActionTextResource.TextIDModuleDescription);
		}

		/// <summary>
		/// Returns the full name of the module.
		/// </summary>
		/// <param name="languageID">An integer used to ensure strings are displayed in the proper language.</param>
		/// <returns>A string representing the full name of the module.</returns>
		public override string GetModuleFullName(int languageID)
		{
			return AddHeaderPolicyActionTextResource.GetText(languageID, AddHeaderPolicyActionTextResource.TextIDModuleFullName);
		}

		#endregion
	}
}
