using System;
using sw_common=PellaLor.Common;
using sw_common_resources_text=PellaLor.Common.Resources.Text;
using sw_common_plugin=PellaLor.Common.Plugin.v1;
using sw_common_plugin_client_filter=PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.CapsLock
{
	/// <summary>
	/// Abstract base class for Caps Lock filter types
	/// </summary>
	public abstract partial class CapsLockFilterBase : sw_common_plugin_client_filter.MailFilter
	{
		#region Constants
		
		/// <summary>
		/// All Caps Lock filters, whatever their mail direction, report this one policy plug-in
		/// group.
		/// </summary>
		private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{79E084BB-FF3E-43EF-B895-9F4587B5E6B2}");

		#endregion

		private readonly CapsLockFilterInformationProvider _informationProvider;
		/// <summary>
		/// Starts out with the default settings, so a filter whose settings never load still works
		/// with 5 words and 40 percent.
		/// </summary>
		private CapsLockFilterSettings _settings = new CapsLockFilterSettings();
		
		#region Constructors

		/// <summary>
		/// Constructs a new instance of the CapsLockFilterBase class, given a CapsLockFilterInformationProvider.
		/// </summary>
		/// <param name="informationProvider">The information provider of the filter.</param>
		protected CapsLockFilterBase(CapsLockFilterInformationProvider informationProvider)
		{
			_informationProvider = informationProvider;
		}
		
		#endregion

		#region MailFilter Overrides

		/// <summary>
		/// Returns the Update Module GUID used for updates.
		/// </summary>
		public override Guid UpdateModuleGUID
		{ get { return(FilterCommonConfiguration.UPDATE_MODULE_GUID); } }

		/// <summary>
		/// Returns the Guid of the FilterPolicy Plugin Group that this
		/// filter belongs to.
		/// </summary>
		public override Guid PolicyPluginGroupGuid
		{ get { return(POLICY_PLUGIN_GROUP_GUID); } }

		/// <summary>
		/// Returns the plug-in information.
		/// </summary>
		public override sw_common_plugin_client_filter.MailFilterInformationProviderBase InformationProvider
		{
			get { return _informationProvider; }
		}

		/// <summary>
		/// This methos is invoked to test the mail for Caps Lok
		/// and set the filter result on the transaction.
		/// </summary>
		/// <param name="transaction">The transaction to process.</param>
		protected override void FilterMessageCallback(sw_common_plugin_client_filter.IMailFilterTransaction transaction)
		{
			// Set to cache indefinately
			transaction.CacheFilterResult = sw_common_plugin_client_filter.MailFilterCacheFilterResultEnum.CacheFilterResult;

			// Retrieve the mail
			sw_common_plugin.IPluginMail mail = transaction.Mail;

			// Create a default result
			sw_common_plugin_client_filter.MailFilterResponseEnum result;
			int numberOfWordsInCaps, numberOfWords;
			float percentageInCaps;

			// Pick HTML body if it exists
			if(mail.HasHtmlBody)
			{
				// The HTML body is sanitized before it is counted, so that markup is not counted
				// as words.
				FilterContent(sw_common.Functions.SanitizeHtmlString(mail.HtmlBody), out result, out numberOfWordsInCaps, out numberOfWords, out percentageInCaps);

				// An HTML body that is not unwanted does not decide the outcome; the plain-text
				// body is still checked.
				if(result == sw_common_plugin_client_filter.MailFilterResponseEnum.Unwanted)
				{
					transaction.FilterResult.Result = result;
					// The reason shows the percentage with two decimals, for example "Found 3
					// words in caps in HTML body out of a total of 7 = 42.86%".
					transaction.FilterResult.Reason = string.Format("Found {0} words in caps in HTML body out of a total of {1} = {2:n2}%", numberOfWordsInCaps, numberOfWords, percentageInCaps);
					return;
				}
			}
			// Plain-text body
			if(mail.HasTextBody)
			{
				FilterContent(mail.TextBody, out result, out numberOfWordsInCaps, out numberOfWords, out percentageInCaps);

				if(result == sw_common_plugin_client_filter.MailFilterResponseEnum.Unwanted)
				{
					transaction.FilterResult.Result = result;
					transaction.FilterResult.Reason = string.Format("Found {0} words in caps in Plain body out of a total of {1} = {2:n2}%", numberOfWordsInCaps, numberOfWords, percentageInCaps);
					return;
				}
			}

			// Reached only when neither body was found unwanted, including mail with no body at
			// all.
			transaction.FilterResult.Result = sw_common_plugin_client_filter.MailFilterResponseEnum.Accepted;
		}

		#endregion

		#region IModuleDescription Members

		/// <summary>
		/// Returns the description of the plug-in.
		/// </summary>
		/// <param name="languageID">The current language selected.</param>
		/// <returns>The description of the plug-in.</returns>
		public override string GetModuleDescription(int languageID)
		{ return(CapsLockFilterTextResource.GetText(languageID, CapsLockFilterTextResource.TextIDModuleDescription)); }

		/// <summary>
		/// Returns the full name of the plug-in.
		/// </summary>
		/// <param name="languageID">The current language selected.</param>
		/// <returns>The full name of the plug-in.</returns>
		public override string GetModuleFullName(int languageID)
		{ return(CapsLockFilterTextResource.GetText(languageID, CapsLockFilterTextResource.TextIDModuleFullName)); }
		
		#endregion

		#region ISettingsAccess Overrides
		/// <summary>
		/// Causes the settings to be reloaded.
		/// </summary>
		protected override void LoadSettingsCallback(sw_common_plugin_client_filter.IMailFilterSettings settings)
		{ LoadSettingsCallback(settings as CapsLockFilterSettings); }

		/// <summary>
		/// Settings of another type arrive here as null and are ignored, so the previous settings
		/// stay in force.
		/// </summary>
		private void LoadSettingsCallback(CapsLockFilterSettings settings)
		{
			if(settings != null)
				_settings = settings;
		}
		
		#endregion

		#region ICache Members

		/// <summary>
		/// Empty function since we don't use any cache
		/// </summary>
		public override void ClearCache()
		{ }

		#endregion

	}
}
